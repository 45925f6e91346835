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
    /// Three-column help layout: property name, description and mandatory flag.
    /// </summary>
    public static class DCTHelpDataSetColumn
    {
          #region PropertyName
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
            public readonly static string Header =  ExtensionsTr.Translate("Property Name", true);
        }
        #endregion

          #region Description
        /// <summary>
        /// TEXT column, not STRING, so the descriptions it holds may be long.
        /// </summary>
        public static class Description
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Description";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Text;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 1;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Description", true);
        }
        #endregion 

          #region Mandatory
        /// <summary>
        /// BOOLEAN column at position 2.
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
    }
}
