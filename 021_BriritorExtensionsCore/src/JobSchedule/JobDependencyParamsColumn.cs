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
    /// Column layout for the job dependency parameter grid, two columns.
    /// </summary>
    public static class JobDependencyParamsColumn
    {
        #region Job Schedule Name
        /// <summary>
        /// Uses the internal name "Name", the same as the schedule grids.
        /// </summary>
        public static class JobScheduleName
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

    }
}
