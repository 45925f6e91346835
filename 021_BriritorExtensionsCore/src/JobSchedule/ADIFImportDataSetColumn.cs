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
    /// Column layout for the import parameter grid, five columns at positions 0 to 4.
    /// </summary>
    public static class ADIFImportDataSetColumn
    {
      
        #region ParameterName
        /// <summary>
        /// The parameter name sits at position 0 and identifies the row.
        /// </summary>
        public static class ParameterName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ParameterName";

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
            public readonly static string Header = ExtensionsTr.Translate("Parameter Name", true);
        }
        #endregion

        #region ParameterType
        public static class ParameterType
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ParameterType";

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
            public readonly static string Header = ExtensionsTr.Translate("Parameter Type", true);
        }
        #endregion

        #region Mandatory
        /// <summary>
        /// BOOLEAN column at position 2. Its cells must hold boolean values, not text.
        /// </summary>
        public static class Mandatory
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Mandatory";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Mandatory", true);
        }
        #endregion

        #region ParameterDefaultValue
        /// <summary>
        /// Shown next to ParameterValue, at position 4, so the default and the entered value appear
        /// side by side.
        /// </summary>
        public static class ParameterDefaultValue
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ParameterDefaultValue";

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
            public readonly static string Header = ExtensionsTr.Translate("Parameter Default Value", true);
        }
        #endregion

        #region ParameterValue
        /// <summary>
        /// The last column, at position 4.
        /// </summary>
        public static class ParameterValue
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ParameterValue";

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
            public readonly static string Header = ExtensionsTr.Translate("Parameter Value", true);
        }
        #endregion
    }
}
