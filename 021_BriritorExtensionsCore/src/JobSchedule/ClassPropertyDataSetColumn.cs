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
    /// Two-column property selection layout. Its headers are translated with false as the second
    /// argument, unlike most other layouts here, which pass true.
    /// </summary>
    public static class ClassPropertyDataSetColumn
    {
       
        #region Property Name
        /// <summary>
        /// Translated with the second argument false, unlike DCTHelpDataSetColumn.PropertyName,
        /// which passes true for the same text.
        /// </summary>
        public static class PropertyName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "PropertyName";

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
            public readonly static string Header = ExtensionsTr.Translate("Property Name", false);
        }
        #endregion

        #region Include
        /// <summary>
        /// BOOLEAN column at position 1.
        /// </summary>
        public static class Include
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Include";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 1;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Include", false);
        }
        #endregion

    }
}
