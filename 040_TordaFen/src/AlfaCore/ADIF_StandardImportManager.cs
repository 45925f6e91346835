/*
 * Turns an uploaded Excel workbook, or a ZIP of workbooks, into pending import jobs and later runs
 * each job. PrepareImport writes the upload into a new GUID-named temp folder and unpacks a ZIP
 * there. It checks each top-level file's type and embedded watermark through CreateImportJob, and
 * RegisterJobs inserts one row per valid file, content included. Execute on a job reads that
 * content back by its UID, runs a generic or named import scheme, and CompleteJob writes SUCCESS
 * or ERROR. Inserts and status updates share the static LockObject and each runs in its own
 * database transaction.
 */
using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	/// Standard import management
	public class ADIF_StandardImportManager
	{
		/// <summary>
		/// Written into each inserted job row as the submitting user.
		/// </summary>
		protected string userName = "";
		/// <summary>
		/// Full path of the GUID folder made by PrepareImport; empty until then, which DeleteTmpDir
		/// and EmptyTmpDir treat as nothing to remove.
		/// </summary>
		protected string tmpDir = "";
		protected string fileName = "";
		protected AlfaModelSource ms;
		/// <summary>
		/// Split on spaces into .XLSX, .XLSM and .ZIP and compared against the upper-cased
		/// extension, so "report.xlsx" passes and "report.csv" is rejected.
		/// </summary>
		private static AlfaStrArray fileExts = new AlfaStrArray(".XLSX .XLSM .ZIP", ' ');
		/// <summary>
		/// Holds every job built by PrepareImport, valid or not; RegisterJobs writes only those
		/// whose Error is None.
		/// </summary>
		protected ADIF_StandardImportJobArray importJobFiles = new ADIF_StandardImportJobArray();
		public static string ImportJobTable = "SAAS_IMPORT_JOB";
		/// <summary>
		/// RegisterJobs writes PENDING; CompleteJob writes SUCCESS or ERROR and never updates a row
		/// already marked EXECUTION_FORCEFULLY_TERMINATED.
		/// </summary>
		public static string JOBSTATUS_PENDING = "PENDING";
		public static string JOBSTATUS_ERROR = "ERROR";
		public static string JOBSTATUS_SUCCESS = "SUCCESS";
		public static string JOBSTATUS_EXECUTION_FORCEFULLY_TERMINATED = "EXECUTION_FORCEFULLY_TERMINATED";
		/// <summary>
		/// Shared by RegisterJobs and CompleteJob so job inserts and status updates in this process
		/// do not interleave.
		/// </summary>
		public static readonly object LockObject = new object();
		/// Constructor from model source and user name
		public ADIF_StandardImportManager(AlfaModelSource aMS, string aUserName)
		{
			ms = aMS;
			userName = aUserName;
		}
		/// Prepare import
		public string PrepareImport(string aFileName, string aComments, byte[] aContent)
		{
			FileInfo fi = new FileInfo(aFileName);
			string ext = fi.Extension.ToUpperInvariant();
			if (!fileExts.Contains(ext))
			{
				throw new AlfaException(Tr.Translate("Invalid import file type. Expected types are ZIP, XLSX or XLSM files."));
			}
			// Directory parts of the given name are dropped so the upload lands directly inside
			// the new temp folder.
			fileName = Path.GetFileName(aFileName);
			tmpDir = CreateTmpDir();
			string filePath = Path.Combine(tmpDir, fileName);
			fi = new FileInfo(filePath);
			FileStream fiStream = null;
			try
			{
				fiStream = fi.Create();
				// A failure here, including a null content array, is logged, the temp folder is
				// removed and the exception is rethrown.
				fiStream.Write(aContent, 0, aContent.Length);
				fiStream.Flush();
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex, false, nameof(PrepareImport), "C:\\a\\1\\s\\Core\\TordaFen\\ADIF\\ADIF_StandardImportServer.cs", 202);
				DeleteTmpDir();
				throw;
			}
			finally
			{
				if (fiStream != null)
				{
					fiStream.Close();
				}
				fiStream = null;
			}
			try
			{
				// Only a ZIP is unpacked; a workbook upload stays as the single file in the
				// folder.
				if (fi.Extension.Equals(".ZIP", StringComparison.InvariantCultureIgnoreCase))
				{
					try
					{
						ZipUtils.ExtractZipFile(filePath, tmpDir, false, "");
					}
					catch (Exception ex2)
					{
						LogHelper.WriteDebug(LogSubjects.ADIF, ex2.Message, ex2, false, nameof(PrepareImport), "C:\\a\\1\\s\\Core\\TordaFen\\ADIF\\ADIF_StandardImportServer.cs", 219);
						// Any extraction error is logged and replaced by one generic message for
						// the user.
						throw new AlfaCoreException(Tr.Translate("ZIP file is corrupted"));
					}
					finally
					{
						// The archive itself is deleted whether or not extraction worked, so the
						// scan below sees only extracted files.
						fi.Delete();
					}
				}
				DirectoryInfo di = new DirectoryInfo(tmpDir);
				// GetFiles without a pattern lists only the folder's top level, so files inside
				// subfolders of a ZIP never become jobs.
				FileInfo[] files = di.GetFiles();
				for (int i = 0; i < files.Length; i++)
				{
					// FileInfo.Delete fails on read-only files, so the flag is cleared to let the
					// folder be cleaned up later.
					if (files[i].IsReadOnly)
					{
						files[i].IsReadOnly = false;
					}
					ADIF_StandardImportJob impJob = CreateImportJob(files[i]);
					if (impJob != null)
					{
						impJob.Comment = aComments;
						importJobFiles.Add(impJob);
					}
				}
				// Reached, for example, when a ZIP holds only folders or nothing at all.
				if (importJobFiles.Count == 0)
				{
					throw new AlfaException(Tr.Translate("No files found for import."));
				}
				// When every file failed, their messages are joined with CRLF into one exception;
				// two rejected files give a two-line message.
				if (importJobFiles.CountWithoutError == 0)
				{
					string text = "";
					for (int i = 0; i < importJobFiles.Count; i++)
					{
						if (text != "")
						{
							text += "\r\n";
						}
						text += importJobFiles[i].ErrorMessage;
					}
					throw new AlfaException(text);
				}
				// With at least one valid file, the result has one line per file: an acceptance
				// note for valid ones and the error text for the rest.
				AlfaStrArray msgs = new AlfaStrArray();
				for (int i = 0; i < importJobFiles.Count; i++)
				{
					fi = new FileInfo(importJobFiles[i].FileName);
					if (importJobFiles[i].Error == ADIF_StandardImportError.None)
					{
                        string impFileMsg = string.Format(Tr.Translate("File {0} is accepted for import."), fi.Name);
						msgs.Add(impFileMsg);
                        continue;
					}
					msgs.Add(importJobFiles[i].ErrorMessage);
				}
				// Runs only after validation passed, so a rejected upload leaves no rows in the
				// job table.
				RegisterJobs();
				return msgs.ToString();
			}
			catch (Exception ex3)
			{
				// Every failure above, the validation exceptions included, removes the temp folder
				// before rethrowing.
				LogHelper.WriteDebug(LogSubjects.ADIF, ex3.Message, ex3, false, nameof(PrepareImport), "C:\\a\\1\\s\\Core\\TordaFen\\ADIF\\ADIF_StandardImportServer.cs", 273);
				DeleteTmpDir();
				throw;
			}
		}
		/// Create import job
		private ADIF_StandardImportJob CreateImportJob(FileInfo fi)
		{
			// Records the first problem found; the Error setter fills in the matching message, and
			// a job is returned on every path.
			string ext = fi.Extension.ToUpperInvariant();
			ADIF_StandardImportJob job = new ADIF_StandardImportJob(fi.FullName);
			if (ext != ".XLSX" && ext != ".XLSM")
			{
				// For example a .txt inside a ZIP gets Import_InvalidFileType but still appears in
				// the job list and the returned messages.
				job.Error = ADIF_StandardImportError.Import_InvalidFileType;
				return job;
			}
			try
			{
				job.WaterSign = ADIF_ExcelConnector.ReadWaterSign(fi.FullName);
			}
			catch (Exception ex)
			{
				// ErrorMessage is set after Error because the Error setter overwrites it; this
				// keeps the file name and the reader's own message.
				job.Error = ADIF_StandardImportError.Import_InvalidFileFormat;
				job.ErrorMessage = fi.Name + " " + ex.Message;
				return job;
			}
			if (job.WaterSign == null)
			{
				job.Error = ADIF_StandardImportError.Import_NoWaterSign;
				return job;
			}
			string type = job.WaterSign.Root.GetAttribute("Type");
			if (string.IsNullOrEmpty(type))
			{
				job.Error = ADIF_StandardImportError.Import_NoWaterSign;
				return job;
			}
			// No return here: an invalid Type is never "Specific", so the next check cannot
			// replace this error and the job leaves with Import_InvalidWaterSign.
			if (!job.IsValidImportType)
			{
				job.Error = ADIF_StandardImportError.Import_InvalidWaterSign;
			}
			// Specific jobs need an ImportScheme name, which GetScheme later looks up; Generic
			// jobs build their scheme from the watermark.
			if (string.IsNullOrEmpty(job.WaterSign.Root.GetAttribute("ImportScheme")) && type == "Specific")
			{
				job.Error = ADIF_StandardImportError.Import_NoWaterSign;
				return job;
			}
			return job;
		}
		private void RegisterJobs()
		{
			// flag turns true only after ApplyChanges, so EndTransactionInternal learns whether
			// every insert succeeded.
			lock (LockObject)
			{
				AlfaDbWriter writer = null;
				ms.DB.StartTransactionInternal();
				bool flag = false;
				try
				{
					writer = ms.DB.CreateWriter(DbWriteOperation.Insert);
					writer.Open(ImportJobTable);
					for (int i = 0; i < importJobFiles.Count; i++)
					{
						ADIF_StandardImportJob impJob = importJobFiles[i];
						if (impJob.Error == ADIF_StandardImportError.None)
						{
							FileInfo fi = new FileInfo(impJob.FileName);
							writer.AddRecord();
							// Fields go by position: 0 new "RPC_" id, 1 user, 2 UTC submit time, 3
							// file name, 4 comment, 5 watermark XML, 6 file bytes, 7 status.
							writer.PutStringField(0, "RPC_" + AlfaGuid.New());
							writer.PutStringField(1, userName);
							writer.PutDateTimeField(2, DateTime.Now.ToUniversalTime());
							writer.PutStringField(3, fi.Name);
							writer.PutStringField(4, impJob.Comment);
							writer.PutStringField(5, impJob.WaterSign.Root.OuterXml);
							// The buffer holding the whole file is disposed as soon as the blob
							// field is written.
							using (AlfaBuffer aBuffer = ReadFileContent(impJob))
							{
								writer.PutBlobField(6, aBuffer);
							}
							writer.PutStringField(7, JOBSTATUS_PENDING);
						}
					}
					writer.ApplyChanges();
					flag = true;
				}
				finally
				{
					if (writer != null)
					{
						// Closed before the transaction ends, on success and on failure.
						writer.Close();
					}
					ms.DB.EndTransactionInternal(flag);
				}
			}
		}
		private AlfaBuffer ReadFileContent(ADIF_StandardImportJob anImpFile)
		{
			// Reads the whole file into one array sized from its length and wraps it at offset 0.
			FileInfo fi = new FileInfo(anImpFile.FileName);
			FileStream fiStream = fi.OpenRead();
			byte[] aContent = new byte[fi.Length];
			try
			{
				fiStream.Read(aContent, 0, (int)fi.Length);
			}
			finally
			{
				fiStream.Close();
			}
			return new AlfaBuffer(aContent)
			{
				Offset = 0
			};
		}
		/// Create temp dirctory
		private string CreateTmpDir()
		{
			// A fresh GUID gives a unique folder name; the trailing backslash lets it be appended
			// to TmpPhysicalPath.
			string text = AlfaGuid.New() + "\\";
			DirectoryInfo directoryInfo = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath + text);
			// If that folder already exists, its files and the folder are removed first so the
			// caller gets an empty directory.
			if (directoryInfo.Exists)
			{
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					fileInfo.Delete();
				}
				directoryInfo.Delete(recursive: true);
			}
			directoryInfo = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath);
			directoryInfo = directoryInfo.CreateSubdirectory(text);
			return directoryInfo.FullName;
		}
		/// Delete temptory directory
		private void DeleteTmpDir()
		{
			try
			{
				// Nothing to remove before CreateTmpDir has run.
				if (string.IsNullOrEmpty(tmpDir))
				{
					return;
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(tmpDir);
				if (directoryInfo.Exists)
				{
					FileInfo[] files = directoryInfo.GetFiles();
					foreach (FileInfo fileInfo in files)
					{
						fileInfo.Delete();
					}
					directoryInfo.Delete(recursive: true);
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged so that cleanup inside a catch block cannot replace the
				// exception being rethrown.
				LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex, false, "DeleteTmpDir", "C:\\a\\1\\s\\Core\\TordaFen\\ADIF\\ADIF_StandardImportServer.cs", 406);
			}
		}
		/// Empty tmp directory
		private void EmptyTmpDir()
		{
			try
			{
				if (string.IsNullOrEmpty(tmpDir))
				{
					return;
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(tmpDir);
				if (directoryInfo.Exists)
				{
					// Unlike DeleteTmpDir, this removes only top-level files and keeps the folder.
					FileInfo[] files = directoryInfo.GetFiles();
					foreach (FileInfo fileInfo in files)
					{
						fileInfo.Delete();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex, false, "EmptyTmpDir", "C:\\a\\1\\s\\Core\\TordaFen\\ADIF\\ADIF_StandardImportServer.cs", 425);
			}
		}
	}
	/// Standard import job class
	public class ADIF_StandardImportJob
	{
		/// <summary>
		/// Must be set through UID before Execute: the download and the status update find the
		/// table row by it.
		/// </summary>
		private string uid = "";
		private string userName = "";
		private string fileName = "";
		private string comment = "";
		private ADIF_WaterSign waterSign;
		private ADIF_StandardImportError error;
		private string errorMsg = "";
		/// <summary>
		/// Folder passed to Execute; the stored file is written there and the import runs in it.
		/// </summary>
		private string tmpDir = "";
		/// Constructor from file name
		public ADIF_StandardImportJob(string aFileName)
		{
			fileName = aFileName;
		}
		/// Uid
		public string UID
		{
			get
			{
				return uid;
			}
			set
			{
				uid = value;
			}
		}
		/// User who submitted the job
		public string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				userName = value;
			}
		}
		/// File name
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}
		/// Commments
		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}
		/// Water sign
		public ADIF_WaterSign WaterSign
		{
			get
			{
				return waterSign;
			}
			set
			{
				waterSign = value;
			}
		}
		/// Error code
		public ADIF_StandardImportError Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
				// Setting an error code also regenerates ErrorMessage, replacing any text set
				// earlier.
				SetErrorMessage(value);
			}
		}
		/// Error message
		public string ErrorMessage
		{
			get
			{
				return errorMsg;
			}
			set
			{
				errorMsg = value;
			}
		}
		/// Is this a valid type
		public bool IsValidImportType
		{
			// Only an exact-case "Generic" or "Specific" counts; "generic" or a missing watermark
			// gives false.
			get
			{
				if (waterSign == null)
				{
					return false;
				}
				string attribute = waterSign.Root.GetAttribute("Type");
				if (!string.IsNullOrEmpty(attribute) && (attribute.Equals("Generic") || attribute.Equals("Specific")))
				{
					return true;
				}
				return false;
			}
		}
		/// Set error message from error code
		public void SetErrorMessage(ADIF_StandardImportError anError)
		{
			FileInfo fi = new FileInfo(fileName);
			// Both watermark errors share one message; None and any other code clear the text.
			switch (anError)
			{
			case ADIF_StandardImportError.Import_InvalidFileType:
                {
                    errorMsg = String.Format(Tr.Translate("File {0} has invalid type. Expected types are XLSX or XLSM."), fi.Name);
					break;
                }	
			case ADIF_StandardImportError.Import_InvalidFileFormat:
                {
                    errorMsg = String.Format(Tr.Translate("File {0} has invalid format."), fi.Name);
                    break;
                }	
			case ADIF_StandardImportError.Import_NoWaterSign:
			case ADIF_StandardImportError.Import_InvalidWaterSign:
                {
                    errorMsg = String.Format(Tr.Translate("File {0} was either not generated by export or has been manipulated by the user."), fi.Name);
                    break;
                }	
			default:
				errorMsg = "";
				break;
			}
		}
		/// Execute job
		public void Execute(AlfaModelSource aMS, string aTmpDir)
		{
			// Import failures do not escape: any exception becomes ExitCode 1 plus its text and
			// still goes through CompleteJob, so the row is updated either way.
			tmpDir = aTmpDir;
			// Create new RPC object
			RemoteProcedureCall aRPC = new RemoteProcedureCall();
			aRPC.Uid = uid;
			aRPC.IsRemote = false;
			try
			{
				string type = WaterSign.GetAttribute("Type");
				ADIF_ImportScheme imp_scheme = null;
				// Generic schemes are built from the watermark; any other type is loaded by name
				// from TORLAFEN_ADIF_SCHEME.
				if (type.Equals("Generic", StringComparison.InvariantCultureIgnoreCase))
				{
					imp_scheme = ADIF_SchemeManager.CreateGenericImportScheme(aMS, fileName, waterSign);
				}
				else
				{
					imp_scheme = GetScheme(aMS);
					imp_scheme.FileName = fileName;
				}
				// Both branches carry the watermark XML on the scheme.
				imp_scheme.WaterSign = waterSign.Root.OuterXml;
				// execute import
				DownloadImportFile(aMS);
				imp_scheme.Init(aMS);
				ADIF_Import importProcess = new ADIF_Import();
				importProcess.SetContext(aMS.Context);
				importProcess.TempDir = tmpDir;
				// The import must not delete tmpDir, which belongs to the caller that passed it
				// in.
				importProcess.ShouldDeleteTempDir = false;
				ADIF_Arguments imp_args = new ADIF_Arguments();
				imp_args.Guid = AlfaGuid.New();
				imp_args.Verbose = false;
				imp_args.DeleteSchemeAfterUse = false;
				imp_args.DeleteImportZip = false;
				// The arguments reach the import only as XML on the call object.
				aRPC.Arg = imp_args.GetXml();
				importProcess.DoWebImport(aRPC, imp_scheme);
				CompleteJob(aMS, aRPC);
			}
			catch (Exception exp)
			{
				exp = ADIF_Process.GetException(exp);
				// ExitCode 1 is what CompleteJob checks in order to write ERROR with this text.
				aRPC.ExitCode = 1;
				aRPC.Error = ADIF_SchemeManager.GetExceptionText(exp);
				CompleteJob(aMS, aRPC);
			}
		}
		/// Download import file to temp directory
		private void DownloadImportFile(AlfaModelSource aMS)
		{
			// The UID is escaped with GetSqlString before it goes into the query.
			string sql = $"SELECT FILECONTENT FROM {ADIF_StandardImportManager.ImportJobTable} WHERE A_UID = '{AlfaSql.GetSqlString(uid)}'";
			object binaryContent = aMS.DB.ExecuteScalar(sql);
			// A missing row and a cleared FILECONTENT look the same; since CompleteJob sets
			// FILECONTENT to NULL, running a finished job again ends here.
			if (binaryContent == null || binaryContent is DBNull)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot find the document."));
			}
			byte[] blobContent = (byte[])binaryContent;
			FileInfo fi = new FileInfo(Path.Combine(tmpDir, fileName));
			FileStream fiStream = null;
			try
			{
				fiStream = fi.Create();
				fiStream.Write(blobContent, 0, blobContent.Length);
				fiStream.Flush();
			}
			finally
			{
				if (fiStream != null)
				{
					fiStream.Close();
				}
			}
		}
		/// Gets import scheme from database
		private ADIF_ImportScheme GetScheme(AlfaModelSource aMS)
		{
			string impSchemeName = waterSign.Root.GetAttribute("ImportScheme");
			// An empty scheme name fails before any query is made.
			if (string.IsNullOrEmpty(impSchemeName))
			{
				throw new AlfaException(Tr.Translate("Undefined import scheme."));
			}
			string sql = $"SELECT {ADIF_SchemeManager.GetProps(aMS)} FROM ALFA_ADIF_SCHEME WHERE NAME = '{AlfaSql.GetSqlString(impSchemeName)}'";
			AlfaDataSet ds = aMS.GetDataSetSql(sql);
			// When several schemes share the name, row 0 is used.
			if (ds.Count > 0)
			{
				ADIF_ImportScheme impScheme = new ADIF_ImportScheme();
				impScheme.GetFromDataSet(ds, 0);
				return impScheme;
			}
			throw new AlfaException(string.Format(Tr.Translate("Cannot find import scheme {0}."), impSchemeName));
		}
		/// Complete a job and set results
		private void CompleteJob(AlfaModelSource aMS, RemoteProcedureCall aRPC)
		{
			lock (ADIF_StandardImportManager.LockObject)
			{
				// ExitCode 1 writes ERROR with the message and any other value writes SUCCESS;
				// both record a UTC RUNTIME and clear FILECONTENT.
				aMS.DB.StartTransactionInternal();
				bool flag = false;
				try
				{
					AlfaDbDriverType driverType = aMS.DB.DriverType;
					string aSqlCmd;
					if (aRPC.ExitCode == 1)
					{
						// Placeholders: {0} table, {1} message, {2} time, {3} UID, {4} ERROR, {5}
						// the terminated status that the WHERE clause keeps from being
						// overwritten.
						aSqlCmd = string.Format("UPDATE {0} SET JOBSTATUS = '{4}', MESSAGE = '{1}', RUNTIME = {2}, FILECONTENT = NULL  WHERE A_UID = '{3}' AND JOBSTATUS != '{5}'", ADIF_StandardImportManager.ImportJobTable, AlfaSql.GetSqlString(aRPC.Error), AlfaSql.GetDateTimeSql(DateTime.Now.ToUniversalTime(), driverType), AlfaSql.GetSqlString(aRPC.Uid), ADIF_StandardImportManager.JOBSTATUS_ERROR, ADIF_StandardImportManager.JOBSTATUS_EXECUTION_FORCEFULLY_TERMINATED);
					}
					else
					{
						aSqlCmd = string.Format("UPDATE {0} SET JOBSTATUS = '{3}', RUNTIME = {1}, FILECONTENT = NULL WHERE A_UID = '{2}' AND JOBSTATUS != '{4}'", ADIF_StandardImportManager.ImportJobTable, AlfaSql.GetDateTimeSql(DateTime.Now.ToUniversalTime(), driverType), AlfaSql.GetSqlString(aRPC.Uid), ADIF_StandardImportManager.JOBSTATUS_SUCCESS, ADIF_StandardImportManager.JOBSTATUS_EXECUTION_FORCEFULLY_TERMINATED);
					}
					aMS.DB.ExecuteSql(aSqlCmd);
					flag = true;
				}
				finally
				{
					aMS.DB.EndTransactionInternal(flag);
				}
			}
		}
	}
	/// Standard import job array class
	public class ADIF_StandardImportJobArray : AlfaObjectArray
	{
		/// Constructor
		public ADIF_StandardImportJobArray()
			: base(2)
		{
		}
		/// Constructor from size
		public ADIF_StandardImportJobArray(int aSize)
			: base(aSize)
		{
		}
		/// Item by index
		public new ADIF_StandardImportJob this[int index]
		{
			get
			{
				return (ADIF_StandardImportJob)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		/// Count without error
		public int CountWithoutError
		{
			get
			{
				// PrepareImport treats a zero here as every file having failed and rejects the
				// upload.
				int nRes = 0;
				for (int i = 0; i < Count; i++)
				{
					if (this[i].Error == ADIF_StandardImportError.None)
					{
						nRes++;
					}
				}
				return nRes;
			}
		}
	}
}
