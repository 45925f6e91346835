using System;
using System.Data;

using ITPlan;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Exceptions;

using AlfaCore;
using ITPlanSolution;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Internal layout for the document selection grid. Unlike the other layouts, its headers come
    /// from SolTr.Translate with a single argument, not from ExtensionsTr.
    /// </summary>
    internal static class IDOCDataSetColumn_UI
    {
        #region Type
        public static class IDOCType_UI
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Type";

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
            public readonly static string Header = SolTr.Translate("Type");
        }
        #endregion

        #region Name
        public static class IDOCName_UI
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
            public readonly static string Header = SolTr.Translate("Name");
        }
        #endregion

        #region Select
        /// <summary>
        /// BOOLEAN column at position 2, holding the selection checkbox.
        /// </summary>
        public static class IDOCSelect_UI
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Select";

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
            public readonly static string Header = SolTr.Translate("Select");
        }
        #endregion
    }
}
