using System;
using System.Diagnostics;

namespace ElleVik
{
    /// <summary>
    /// Writes messages to the Windows Application Event Log.
    /// </summary>
    public static class WindowsApplicationEventLog
    {
        /// <summary>
        /// Write messages to the Application Event Log
        /// </summary>
        /// <param name="logMessage">Message to write</param>
        /// <param name="logEntryType">Type of Information inEventLogEntry</param>
        /// <param name="eventId">Event identifier</param>
        public static void WriteToApplicationEventLog(string logMessage,
            EventLogEntryType logEntryType, int eventId)
        {
            try
            {
                // The message is cut to at most 31839 characters so that it fits within the limit
                // on a single event log entry.
                EventLog.WriteEntry("Application",
                    ((logMessage.Length < 31839) ? logMessage : logMessage.Substring(0, 31839)),
                    logEntryType, eventId);
            }
            catch
            {
                Console.WriteLine("Unable to write to Windows Event Log");
            }
        }

    }
}
