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
    /// Two-column parameter layout. Both internal names carry the "@" prefix.
    /// </summary>
    public static class EvleViaParamsColumn
    {
        #region JobClass
        /// <summary>
        /// The "@" prefix is part of the stored column name.
        /// </summary>
        public static class JobClass
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "@JobClass";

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
            public readonly static string Header = ExtensionsTr.Translate("Job Class", true);
        }
        #endregion

        #region OptionalArgs
        /// <summary>
        /// Position 1, just after JobClass. The "@" prefix is part of the name.
        /// </summary>
        public static class OptionalArgs
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "@OptionalArgs";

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
            public readonly static string Header = ExtensionsTr.Translate("Optional Arguments", true);
        }
        #endregion
    }
}
