using System;
using System.Data;

using ITPlan;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Exceptions;

using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Three-column layout. Every header equals its internal name and is not translated.
    /// </summary>
    public static class DCTDColumnInfo
    {
        #region DCTDRef
        /// <summary>
        /// The class is called DCTDRef, but the stored column name is "DCTRef", without the second
        /// D.
        /// </summary>
        public static class DCTDRef
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "DCTRef";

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
            public readonly static string Header = "DCTRef";
        }
        #endregion

        #region DCTDName
        public static class DCTDName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "DCTDName";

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
            public readonly static string Header = "DCTDName";
        }
        #endregion

        #region DCTDCaption
        /// <summary>
        /// Position 2, after the reference (0) and the name (1).
        /// </summary>
        public static class DCTDCaption
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "DCTDCaption";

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
            public readonly static string Header = "DCTDCaption";
        }
        #endregion
    }
}
