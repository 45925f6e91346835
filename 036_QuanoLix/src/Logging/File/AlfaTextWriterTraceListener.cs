/*
 * Writes trace events to a log file whose writer is kept in static fields, so every instance in
 * the process shares one file. The first EnsureTextWriter call creates a LogFileNameBuilder and
 * takes the file name from it; later calls ask the builder whether to roll over. On rollover the
 * current file is closed and renamed with a GUID or timestamp suffix, and a fresh file is opened
 * under the original name. The renamed file is then zipped and deleted on a background task.
 * TraceEvent repeats this check before each event under one static lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace QuanoLix.Logging.File
{
    /// <summary>
    /// Özel bir TraceListener (ya da TextWriterTraceListenerImp) sınıfı
    /// örneğin:
    ///     AlfaTextWriterTraceListener("D:/trace.log", "AppOperation", "Timestamp", logMaxFileSize, logMaxTime);
    /// </summary>
    public class AlfaTextWriterTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// Registry that the active writer is added to when opened and removed from on rollover.
        /// </summary>
        private static readonly StaticResourceManager ResourceManager = new StaticResourceManager();
        /// <summary>
        /// Guards swapping the shared writer and, in TraceEvent, the whole check-and-write.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static StreamWriter _actualStreamWriter;
        // mevcut txt adı boş başlasın
        private static string _actualLogFileName = "";
        private static string _aliasName;
        private static string _traceFilePath;
        private static int _logMaxTime;
        private static int _logMaxFileSize;
        private static string _logSuffixType;
        private const string _fileExtension = ".log";
        /// <summary>
        /// Created once on the first EnsureTextWriter call and kept for the process; later
        /// constructor arguments do not rebuild it.
        /// </summary>
        private static LogFileNameBuilder _logFileNameBuilder;

        /// <summary>
        /// The base constructor gets its writer from EnsureTextWriter with the raw arguments,
        /// because the static fields below are set only after it returns; TraceEvent then reuses
        /// them.
        /// </summary>
        public AlfaTextWriterTraceListener(string traceFilePath, string aliasName, string logSuffixType, int logMaxFileSize, int logMaxTime)
            : base(EnsureTextWriter(traceFilePath, aliasName, logSuffixType, logMaxFileSize, logMaxTime))
        {
            _logSuffixType = logSuffixType;
            _traceFilePath = traceFilePath;
            _aliasName = aliasName;
            _logMaxTime = logMaxTime;
            _logMaxFileSize = logMaxFileSize;
        }

        /// <summary>
        /// Log dosyasına yazan writer'ı hazırlar; gerekirse dosyayı döndürüp yenisini açar.
        /// </summary>
        /// <returns></returns>
        private static TextWriter EnsureTextWriter(string traceFilePath, string aliasName, string logSuffixType = "Timestamp", int logMaxFileSize = 50, int logMaxTime = 24)
        {
            // bu en başta bir kere yapılır. bundan sonra diğer run lardaki info'lar kullanılacak.
            if (_logFileNameBuilder is null)
            {
                _logFileNameBuilder = new LogFileNameBuilder(traceFilePath, aliasName, logMaxFileSize, logMaxTime);
                _actualLogFileName = _logFileNameBuilder.Init();
            }

            // RollOver is asked on every call; with no writer yet its answer is ignored and the
            // file is simply opened.
            if (!_logFileNameBuilder.RollOver() && _actualStreamWriter is not null)
            {
                return _actualStreamWriter;
            }
            if (_actualStreamWriter is null)
            {
                // Appends to an existing file or creates it; FileShare.ReadWrite lets other
                // handles read and write the file while it is open.
                System.IO.FileStream fileStream = new System.IO.FileInfo(_actualLogFileName).Exists
                            ? new FileStream(_actualLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)
                            : new FileStream(_actualLogFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8, 1024) {AutoFlush = true};

                lock (_lockObject)
                {
                    ResourceManager.AddStream(streamWriter);
                    _actualStreamWriter = streamWriter;
                }
            }
            else
            {
                string suffix;
                // Any suffix type other than GUID, compared case-insensitively, gets a
                // minute-resolution timestamp.
                switch (logSuffixType.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "GUID":
                        suffix = "_" + Guid.NewGuid().ToString();
                        break;
                    case "TIMESTAMP":
                    default:
                        suffix = $"_{DateTime.Now:yyyyMMddHHmm}";
                        break;
                }

                // Drops the last four characters, the length of ".log", then appends suffix and
                // extension: app.log becomes app_<yyyyMMddHHmm>.log.
                string new_FN = _actualLogFileName.Substring(0, _actualLogFileName.Length - 4) + suffix + _fileExtension;

                lock (_lockObject)
                {
                    if (_actualStreamWriter?.BaseStream is not null)
                    {
                        _actualStreamWriter?.Flush();
                    }
                    _actualStreamWriter?.Close();
                    _actualStreamWriter?.BaseStream?.Close();
                    ResourceManager.RemoveStream(_actualStreamWriter);
                    try
                    {
                        // A failed rename is ignored; the writer below then appends to the
                        // unrenamed file, and compressing new_FN fails silently.
                        System.IO.File.Move(_actualLogFileName, new_FN);
                    }
                    catch
                    {
                    }

                    // After a successful move the file no longer exists, so a new one is created
                    // under the original name.
                    System.IO.FileStream fileStream = new System.IO.FileInfo(_actualLogFileName).Exists
                            ? new FileStream(_actualLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)
                            : new FileStream(_actualLogFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                    StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8, 1024) { AutoFlush = true };
                    ResourceManager.AddStream(streamWriter);
                    _actualStreamWriter = streamWriter;
                }
                // Zips in the background so the rotated file does not hold up logging.
                CompressOldFile(new_FN, _fileExtension);
            }

            return _actualStreamWriter;
        }

        private static void CompressOldFile(string oldFileName, string fileExtension)
        {
            if (!String.IsNullOrWhiteSpace(oldFileName) && !String.IsNullOrEmpty(oldFileName))
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Replace swaps every ".log" in the path for ".zip"; the source is deleted
                        // only if compression did not throw, and any error is swallowed.
                        ZipUtils.CompressFile(oldFileName, oldFileName.Replace(fileExtension, ".zip"), null);
                        System.IO.File.Delete(oldFileName);
                    }
                    catch
                    {
                    }
                    
                });
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Checks for rollover before every event, so rotation happens only when something is
            // logged. The shared writer is checked, rotated and written under the one static lock.
            lock (_lockObject)
            {
                // Assigning Writer makes the base class write to the current, possibly rotated,
                // stream.
                Writer = EnsureTextWriter(_traceFilePath, _aliasName, _logSuffixType, _logMaxFileSize, _logMaxTime);
                base.TraceEvent(eventCache, source, eventType, id, message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            Writer.Close();
            base.Dispose(disposing);
            // Clearing the shared writer makes the next EnsureTextWriter call open a fresh one.
            _actualStreamWriter.Dispose();
            _actualStreamWriter = null;
        }
    }
}
