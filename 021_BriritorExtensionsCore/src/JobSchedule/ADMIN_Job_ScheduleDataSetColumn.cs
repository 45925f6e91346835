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
    /// Column layout for the job schedule admin grid, ten columns at positions 0 to 9. Each nested
    /// class pairs the internal column name with its value type, position and header, so all four
    /// must change together when a column moves.
    /// </summary>
    public static class ADMIN_Job_ScheduleDataSetColumn
    {
       
        #region JSType
        /// <summary>
        /// The internal name matches the class name here. The header is translated once, when the
        /// class is first used, because it is a static readonly field.
        /// </summary>
        public static class JSType
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "JSType";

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
            public readonly static string Header = ExtensionsTr.Translate("Type", true);
        }
        #endregion

        #region JSName
        /// <summary>
        /// The internal name is "Name", not "JSName". Code that looks the column up by name must
        /// use the Name constant, not the class name.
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
            public const int Index = 1;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Job Schedule Name", true);
        }
        #endregion

        #region Stereotype
        /// <summary>
        /// The stereotype column sits at position 2 in this grid but at position 1 in the report
        /// and dependency grids, so positions cannot be shared across those layouts.
        /// </summary>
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
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Stereotype", true);
        }
        #endregion

        #region Scheme
        /// <summary>
        /// The value is held under "Scheme", but the header shows "ADIF Scheme".
        /// </summary>
        public static class Scheme
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Scheme";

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
            public readonly static string Header = ExtensionsTr.Translate("ADIF Scheme", true);
        }
        #endregion

        #region NextRunTime
        /// <summary>
        /// DATETIME column. The header text is "Next RunTime", which differs from the "Occurrence
        /// Time" style of the other time headers.
        /// </summary>
        public static class NextRunTime
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "NextRunTime";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.DateTime;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 4;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Next RunTime", true);
        }
        #endregion

        #region State
        /// <summary>
        /// The internal name is "State", but the header reads "Event Status".
        /// </summary>
        public static class State
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "State";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 5;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Event Status", true);
        }
        #endregion

        #region OccurenceTime
        /// <summary>
        /// The spelling "OccurenceTime" in the internal name is part of the column key. Correcting
        /// it here without correcting every reader would break lookups by name; the header uses the
        /// correct spelling.
        /// </summary>
        public static class OccurenceTime
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "OccurenceTime";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.DateTime;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 6;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Occurrence Time", true);
        }
        #endregion

        #region ExecutionTime
        /// <summary>
        /// DATETIME column at position 7. It sits between OccurenceTime (6) and CompletionTime (8),
        /// and the positions must stay consecutive.
        /// </summary>
        public static class ExecutionTime
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ExecutionTime";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.DateTime;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 7;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Execution Time", true);
        }
        #endregion

        #region CompletionTime
        /// <summary>
        /// The last DATETIME column in this layout.
        /// </summary>
        public static class CompletionTime
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "CompletionTime";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.DateTime;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 8;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Completion Time", true);
        }
        #endregion

        #region Message
        /// <summary>
        /// The last column, at position 9. A new column would take position 10.
        /// </summary>
        public static class Message
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Message";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 9;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Message", true);
        }
        #endregion
    }
}
