/*
 * Holds the property names and the logger naming shared by the NLog-based logging classes. It also
 * provides a handler for unhandled application-domain exceptions that writes a fatal entry both
 * through NLog's "System" logger and to NLog's internal logger.
 */
using System;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Common;

#nullable enable

namespace AlfaPsmPresentationInterfaceImpl.Logging
{
    public static class NativeNLogLoggerHelper
    {
        public static string LoggerClassNamePropName = "loggerclass";
        public static string LoggerAlfaTraceIdPropName = "briritortraceid";

        public static string MakeLoggerName(string aSubjectName)
        {
            return "briritorlogger." + aSubjectName;
        }

        public static void LogNLogUnhandledAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            var msg = "Unhandled application domain exception occurred.";

            if (e.ExceptionObject is Exception exxx)
            {
                LogManager.GetLogger("System").Fatal(exxx, msg);
                InternalLogger.Fatal(exxx, msg);
            }
            else
            {
                // An object that is not an exception is appended to the message text through
                // ToString.
                msg += e.ExceptionObject.ToString();

                LogManager.GetLogger("System").Fatal(msg);
                InternalLogger.Fatal(msg);
            }
        }
    }
}
