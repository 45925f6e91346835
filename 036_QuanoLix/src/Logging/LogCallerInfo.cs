using System;

namespace QuanoLix.Logging
{
    /// <summary>
    /// Where a log message comes from: the calling class, method, source file and line, as the
    /// compiler fills them in through the caller-info attributes of the LogHelper write methods.
    /// Every part may be null or empty (LogHelper passes no class name).
    /// </summary>
    [Serializable]
    public class LogCallerInfo
    {
        /// <summary>
        /// Takes the four parts as they are; nothing is checked or trimmed.
        /// </summary>
        public LogCallerInfo(string className, string memberName, string filePath, int lineNumber)
        {
            ClassName = className;
            MemberName = memberName;
            FilePath = filePath;
            LineNumber = lineNumber;
        }

        /// <summary>
        /// Name of the calling class; null when the caller did not name it.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Name of the calling method.
        /// </summary>
        public string MemberName { get; }

        /// <summary>
        /// Source file of the calling method, with its path.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Line of the call within the source file; 0 when unknown.
        /// </summary>
        public int LineNumber { get; }

        public override string ToString()
        {
            string member = string.IsNullOrEmpty(ClassName) ? MemberName : ClassName + "." + MemberName;
            return string.Format("{0} ({1}:{2})", member, FilePath, LineNumber);
        }
    }
}
