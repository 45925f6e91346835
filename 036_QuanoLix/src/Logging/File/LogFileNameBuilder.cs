using System;
using System.IO;

namespace QuanoLix.Logging.File
{
    /// <summary>
    /// Names the log file of a trace listener and tells when it is due to roll over: when the file
    /// reaches the size limit (in megabytes) or has been written to for the time limit (in hours).
    /// The name stays the same across rollovers; the listener moves the full file away first.
    /// </summary>
    public class LogFileNameBuilder
    {
        private const string LogExtension = ".log";
        private readonly string _traceFilePath;
        private readonly string _aliasName;
        private readonly long _maxFileBytes;
        private readonly TimeSpan _maxTime;
        private string _fileName;
        private DateTime _startTime;

        public LogFileNameBuilder(string traceFilePath, string aliasName, int logMaxFileSize, int logMaxTime)
        {
            _traceFilePath = traceFilePath;
            _aliasName = aliasName;
            _maxFileBytes = (long)logMaxFileSize * 1024 * 1024;
            _maxTime = TimeSpan.FromHours(logMaxTime);
        }

        /// <summary>
        /// Builds the file name (the trace file path with the alias before its ".log" extension),
        /// creates its folder and starts the time limit. Returns the name.
        /// </summary>
        public string Init()
        {
            string path = _traceFilePath;
            if (path.EndsWith(LogExtension, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(0, path.Length - LogExtension.Length);
            if (!string.IsNullOrWhiteSpace(_aliasName))
                path += "_" + _aliasName;
            _fileName = path + LogExtension;

            string folder = Path.GetDirectoryName(Path.GetFullPath(_fileName));
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            _startTime = DateTime.Now;
            return _fileName;
        }

        /// <summary>
        /// True when the file has reached its size or time limit; the time limit starts again then.
        /// </summary>
        public bool RollOver()
        {
            var info = new FileInfo(_fileName);
            bool due = (info.Exists && _maxFileBytes > 0 && info.Length >= _maxFileBytes)
                || (_maxTime > TimeSpan.Zero && DateTime.Now - _startTime >= _maxTime);
            if (due)
                _startTime = DateTime.Now;
            return due;
        }
    }
}
