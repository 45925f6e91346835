/*
 * Static helpers for file, stream and logging work. The file writers remove an existing target
 * before writing. Concurrent WriteStreamToFile calls run one at a time through a single shared
 * lock. The logging extensions all end in WriteToLogHelper, which maps a LogHelperType to the
 * matching LogHelper call. The readers that catch exceptions log the message at Error level and
 * return a fallback (an empty string, false or null) instead of throwing.
 */
namespace Briritor.Extensions.Helpers
{
    #region Using...  #3

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;

    using QuanoLix;
    using AlfaCore;

    #endregion Using...  #3

    public static class FileHelper
    {
        #region Fields

        /// <summary>
        /// Taken only by WriteStreamToFile and shared by every call to it, so two calls are
        /// serialised even when they target different files.
        /// </summary>
        private static readonly object _syncLock = new object();

        #endregion Fields

        #region Properties

        /// <summary>
        /// An expression-bodied property, so AlfaRunTimeEnv.TmpPhysicalPath is read again on each
        /// access rather than captured once.
        /// </summary>
        public static string BriritorUserTempPath => AlfaRunTimeEnv.TmpPhysicalPath;

        #endregion Properties

        #region Methods

        public static void DeleteFileIfExists(string fileName)
        {
            // File.Exists returns false for a null or malformed path, so such input is ignored
            // instead of throwing.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Replaces outputFileName with whatever remains in responseSteam. An empty or null name
        /// throws before the lock is taken. A null stream returns without touching any existing
        /// file.
        /// </summary>
        public static void WriteStreamToFile(Stream responseSteam, string outputFileName)

        {
            if (string.IsNullOrEmpty(outputFileName))
            {
                throw new ArgumentNullException(nameof(outputFileName));
            }

            lock (_syncLock)
            {
                if (responseSteam == null)
                {
                    return;
                }

                FileInfo fileInfo = new(outputFileName);

                // delete the file if it exists.
                if (fileInfo.Exists)
                {
                    // File.OpenWrite does not truncate, so without this delete a shorter stream
                    // would leave the tail of the old file behind the new content.
                    fileInfo.Delete();
                }

                // open the stream and write it to the file.
                using Stream fileStream = File.OpenWrite(outputFileName);
                // Copies from the stream's current position, so the caller must rewind it if
                // needed. SaveFileStream, by contrast, seeks to 0 itself.
                responseSteam.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Returns top-level file paths only, without subdirectories, or an empty array when the
        /// directory is missing, so callers can loop without a null check.
        /// </summary>
        public static string[] GetFilesFromDirectory(string directoryPath)
        {
            string[] files = Array.Empty<string>();

            if (Directory.Exists(directoryPath))
            {
                files = Directory.GetFiles(directoryPath);
            }

            return files;
        }

        public static void WriteStringToFile(string strInput, string fileName)
        {
            // A null fileName makes the FileInfo constructor throw before any delete or write
            // happens.
            FileInfo info = new(fileName);

            // delete the file if it exists.
            if (info.Exists)
            {
                info.Delete();
            }

            File.WriteAllText(fileName, strInput);
        }

        /// <summary>
        /// The message goes to logWriter when one is given, and always to LogHelper at Info level
        /// under LogSubjects.All, whatever eEntryType says.
        /// </summary>
        public static void WriteLogs(this string strMessage, IAlfaLogWriter logWriter = null, AlfaLogEntryType eEntryType = AlfaLogEntryType.ERROR, Exception exp = null)
        {
            logWriter?.Write(eEntryType, strMessage);
            WriteToLogHelper(strMessage);
        }

        /// <summary>
        /// Uses the same two outputs as WriteLogs, but the LogHelper side takes the caller's
        /// subject and level, which default to Import and Info.
        /// </summary>
        public static void WriteToADIFAndLogHelper(this string strMessage, IAlfaLogWriter logWriter = null, AlfaLogEntryType eEntryType = AlfaLogEntryType.ERROR, LogSubjects ologSub = LogSubjects.Import, LogHelperType logHelptype = LogHelperType.Info)
        {
            logWriter?.Write(eEntryType, strMessage);
            WriteToLogHelper(strMessage, ologSub, logHelptype);
        }

        public static void WriteToLogHelper(this string strMessage, LogSubjects ologSub = LogSubjects.All, LogHelperType logHelptype = LogHelperType.Info)
        {
            // Info and any value not listed here both fall through to WriteInfo.
            switch (logHelptype)
            {
                case LogHelperType.Warning:
                    {
                        LogHelper.WriteWarning(ologSub, strMessage);
                        break;
                    }

                case LogHelperType.Error:
                    {
                        LogHelper.WriteError(ologSub, strMessage);
                        break;
                    }

                case LogHelperType.Debug:
                    {
                        LogHelper.WriteDebug(ologSub, strMessage);
                        break;
                    }

                case LogHelperType.Info:
                default:
                    {
                        LogHelper.WriteInfo(ologSub, strMessage);
                        break;
                    }
            }
        }

        /// <summary>
        /// Serialises data to JSON with JsonUtils, then uses the same level dispatch as the string
        /// overload. A string receiver binds to the string overload unless checkLevel is passed,
        /// because only this overload takes four arguments.
        /// </summary>
        public static void WriteToLogHelper(this object data, LogSubjects ologSub = LogSubjects.All, LogHelperType logHelptype = LogHelperType.Info, bool checkLevel = false)
        {
            string strMessage = JsonUtils.SerializeObject(data);
            switch (logHelptype)
            {
                case LogHelperType.Warning:
                    {
                        LogHelper.WriteWarning(ologSub, strMessage);
                        break;
                    }

                case LogHelperType.Error:
                    {
                        LogHelper.WriteError(ologSub, strMessage);
                        break;
                    }

                case LogHelperType.Debug:
                    {
                        LogHelper.WriteDebug(ologSub, strMessage);
                        break;
                    }

                case LogHelperType.Info:
                default:
                    {
                        LogHelper.WriteInfo(ologSub, strMessage);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes sInput into a MemoryStream using StreamWriter's default UTF-8 encoding, then
        /// rewinds to position 0 so the caller can read it at once. The writer is flushed but not
        /// disposed, because disposing it would also close the returned stream.
        /// </summary>
        public static Stream GetStreamFromString(this string sInput)
        {
            // convert string to stream
            MemoryStream sStream = new();
            StreamWriter tw = new(sStream);
            tw.Write(sInput);
            tw.Flush();
            sStream.Position = 0;

            return sStream;
        }

        public static string GetStringFromStream(Stream stream)
        {
            string sInput;
            // The rewind returns the whole content whatever the current position was, and it
            // requires a seekable stream.
            stream.Position = 0;
            // Disposing the reader also disposes the stream, so the caller cannot use the stream
            // after this method returns.
            using (StreamReader reader = new(stream))
            {
                sInput = reader.ReadToEnd();
            }
            return sInput;
        }

        /// <summary>
        /// Rewinds the source and relies on FileMode.Create to truncate an existing file, so no
        /// separate delete is needed. It does not take the shared lock.
        /// </summary>
        public static void SaveFileStream(string path, Stream stream)
        {
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            using FileStream fs = new(path, FileMode.Create, FileAccess.Write);
            stream.CopyTo(fs);
        }

        /// <summary>
        /// Returns the dataset's own spelling of a column that matches sColName ignoring case. For
        /// example, "name" against a column "Name" returns "Name". With no match, sColName comes
        /// back unchanged.
        /// </summary>
        public static string GetDBColName(this AlfaDataSet anDataset, string sColName)
        {
            string sDBColName = sColName;

            AlfaStrArray colNames = anDataset.Columns;
            for (int ncol = 0; ncol < colNames.Count; ncol++)
            {
                if (string.Equals(sColName, colNames[ncol], StringComparison.OrdinalIgnoreCase))
                {
                    sDBColName = colNames[ncol];
                    return sDBColName;
                }
            }

            return sDBColName;
        }

        /// <summary>
        /// Only the first match is used. Groups 1 to n are returned trimmed and in order; group 0,
        /// the whole match, is skipped. For example, pattern (\d+)x(\d+) on "size 10x20" gives
        /// ["10","20"]. A group that did not take part in the match adds an empty string.
        /// </summary>
        public static List<string> ExtractStringsFromFormat(this string sSource, string spattern)
        {
            Regex r = new(spattern);
            Match m = r.Match(sSource);

            List<string> theResultList = new();

            for (int i = 1; i < m.Groups.Count; i++)
            {
                theResultList.Add(m.Groups[i].Value.Trim());
            }
            return theResultList;
        }

        /// <summary>
        /// For example, dir/report.csv gives report.csv, .csv (including the dot) and report. The
        /// file does not need to exist.
        /// </summary>
        public static void GetFileNameDetails(this string sFilePath, out string sFileName, out string sFileExt, out string sFileNameWithoutExt)
        {
            FileInfo fi = new(sFilePath);
            sFileName = fi.Name;
            sFileExt = fi.Extension;
            sFileNameWithoutExt = Path.GetFileNameWithoutExtension(fi.Name);
        }

        /// <summary>
        /// replaces ':' with empty strings in the file name
        /// </summary>
        public static string RemoveSpecialCharactersFromFileName(string strInput)
        {
            // A null input throws NullReferenceException.
            return strInput.Replace(":", "");
        }

        /// <summary>
        /// Any read failure is logged at Error level and becomes an empty string, so an empty
        /// result can mean either an empty file or a failed read.
        /// </summary>
        public static string GetFileContent(string sFileName)
        {
            try
            {
                return File.ReadAllText(sFileName);
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromAllExceptions(), logHelptype: LogHelperType.Error);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns false and logs on any failure. iFileSize stays -1 unless the file was opened
        /// first. On success it holds the stream length, and the hash is 32 lowercase hex
        /// characters.
        /// </summary>
        public static bool GetFileHashDetail(this string sFilePath, out long iFileSize, out string sFileMd5Hash)
        {
            iFileSize = -1;
            sFileMd5Hash = string.Empty;
            try
            {
                using MD5 md5 = MD5.Create();

                using FileStream stream = File.OpenRead(sFilePath);
                iFileSize = stream.Length;

                // ComputeHash reads the stream from its start (just opened) to the end.
                byte[] hash = md5.ComputeHash(stream);
                // BitConverter produces "AB-01-..."; removing the dashes and lowering the case
                // turns bytes 0xAB,0x01 into "ab01".
                sFileMd5Hash = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
            catch (Exception x)
            {
                FileHelper.WriteToLogHelper(x.GetCombinedMessageFromAllExceptions(), logHelptype: LogHelperType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The opened FileStream belongs to the returned StreamContent and closes when that content
        /// is disposed. If the open fails, the error is logged and null is returned, so callers
        /// must check for null.
        /// </summary>
        public static StreamContent GetFileStreamContent(this string sFileName)
        {
            try
            {
                return new StreamContent(File.OpenRead(sFileName));
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromAllExceptions(), logHelptype: LogHelperType.Error);
            }

            return null;
        }

        #endregion Methods
    }
}
