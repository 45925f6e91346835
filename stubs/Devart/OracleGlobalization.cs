// Stand-in for Devart dotConnect for Oracle's OracleGlobalization (not served by NuGet): only the
// members this product calls. The settings are applied to every connection opened afterwards
// with ALTER SESSION.
using System.Collections.Generic;

namespace Devart.Data.Oracle
{
    /// <summary>
    /// NLS settings of the application's sessions.
    /// </summary>
    public class OracleGlobalization
    {
        private static readonly object Sync = new object();
        private static OracleGlobalization applicationInfo = new OracleGlobalization();

        public string DateFormat { get; set; }

        public string TimeStampFormat { get; set; }

        public string NumericCharacters { get; set; }

        /// <summary>
        /// A copy of the application's current settings.
        /// </summary>
        public static OracleGlobalization GetApplicationInfo()
        {
            lock (Sync)
            {
                return (OracleGlobalization)applicationInfo.MemberwiseClone();
            }
        }

        public static void SetApplicationInfo(OracleGlobalization info)
        {
            lock (Sync)
            {
                applicationInfo = info == null ? new OracleGlobalization() : (OracleGlobalization)info.MemberwiseClone();
            }
        }

        /// <summary>
        /// The ALTER SESSION statements that put the settings in force.
        /// </summary>
        internal static IEnumerable<string> SessionStatements()
        {
            var info = GetApplicationInfo();
            if (!string.IsNullOrEmpty(info.DateFormat))
            {
                yield return "ALTER SESSION SET NLS_DATE_FORMAT = '" + info.DateFormat.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(info.TimeStampFormat))
            {
                yield return "ALTER SESSION SET NLS_TIMESTAMP_FORMAT = '" + info.TimeStampFormat.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(info.NumericCharacters))
            {
                yield return "ALTER SESSION SET NLS_NUMERIC_CHARACTERS = '" + info.NumericCharacters.Replace("'", "''") + "'";
            }
        }
    }
}
