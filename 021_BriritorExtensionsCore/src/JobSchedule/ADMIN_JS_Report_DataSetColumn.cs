using System;
using System.Data;

using ITPlan;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Exceptions;

using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// Column layout for the job schedule report grid, six columns at positions 0 to 5.
    /// </summary>
    public static class ADMIN_JS_Report_DataSetColumn
    {
       
        #region JSName
        /// <summary>
        /// Same internal name "Name" and header as JSName in the schedule grid, but here it sits at
        /// position 0.
        /// </summary>
        public static class JSName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Name";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 0;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Job Schedule Name", true);
        }
        #endregion

        #region Stereotype
        public static class Stereotype
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Stereotype";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 1;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Stereotype", true);
        }
        #endregion

        #region Success
        /// <summary>
        /// Declared as STRING even though the header suggests a count. Whatever is written into
        /// this column must be text, not an integer.
        /// </summary>
        public static class Success
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Success";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Success", true);
        }
        #endregion

        #region Failed
        /// <summary>
        /// Declared STRING like Success, at position 3.
        /// </summary>
        public static class Failed
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Failed";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 3;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Failed", true);
        }
        #endregion

        #region NoRun
        /// <summary>
        /// Declared STRING, at position 4.
        /// </summary>
        public static class NoRun
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "NoRun";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 4;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("No Run", true);
        }
        #endregion

        #region AvgExecutionTime
        /// <summary>
        /// REAL column. The translated text is suffixed with " [Min]" outside the Translate call,
        /// so the unit label is never translated. For example, "Avg. Execution Time" becomes "Avg.
        /// Execution Time [Min]".
        /// </summary>
        public static class AvgExecutionTime
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "AvgExecutionTime";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Real;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 5;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Avg. Execution Time", true) + " [Min]";
        }
        #endregion
    }
}
