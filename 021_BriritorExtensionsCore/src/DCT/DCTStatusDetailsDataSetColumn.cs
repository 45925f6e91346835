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
    /// Two-column status detail layout. Operation passes false to Translate, while Object passes
    /// true.
    /// </summary>
    public static class DCTStatusDetailsDataSetColumn
    {
        #region Operation
        public static class Operation
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Operation";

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
            public readonly static string Header = ExtensionsTr.Translate("Operation", false);
        }
        #endregion

        #region Object
        /// <summary>
        /// This nested class is named Object. Inside the enclosing class, the system type must be
        /// written as System.Object, or the lowercase keyword object.
        /// </summary>
        public static class Object
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Object";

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
            public readonly static string Header = ExtensionsTr.Translate("Object", true);
        }
        #endregion
    }
}
