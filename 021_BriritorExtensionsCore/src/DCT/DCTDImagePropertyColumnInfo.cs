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
    /// Two-column layout mapping a reference to an image property. The headers are fixed,
    /// untranslated strings.
    /// </summary>
    public static class DCTDImagePropertyColumnInfo
    {
        
        #region AlfaReference
        /// <summary>
        /// Position 0 here, while the "Val"-prefixed AlfaReference in the validation layout sits at
        /// position 2.
        /// </summary>
        public static class AlfaReference
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "AlfaReference";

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
            public readonly static string Header = "AlfaReference";
        }
        #endregion

        #region ImageProperty
        public static class ImageProperty
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ImageProperty";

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
            public readonly static string Header = "ImageProperty";
        }
        #endregion
    }
}
