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
    /// A single-column parameter layout. The internal name starts with "@", unlike the plain names
    /// of the grid columns.
    /// </summary>
    public static class WorkflowParamsColumn
    {

        #region RescanResponsibilityMode
        /// <summary>
        /// The "@" prefix belongs to the column name. Lookups by name must include it.
        /// </summary>
        public static class RescanResponsibilityMode
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "@RescanResponsibilityMode";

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
            public readonly static string Header = ExtensionsTr.Translate("Rescan Responsibility Mode", true);
        }
        #endregion
    }
}
