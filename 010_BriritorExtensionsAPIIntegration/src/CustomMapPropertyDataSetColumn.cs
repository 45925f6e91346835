/*
 * Lists the four columns of the custom property mapping data set, pairing a translated Header with
 * each column's Name, value type and position. Indices run from 0 to 3 in declaration order.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class CustomMapPropertyDataSetColumn
    {
        public static class PropertyName
        {
            public static readonly string Header = ExtensionsTr.Translate("Property Name");
            public const string Name = "PropertyName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }
        public static class Path
        {
            public static readonly string Header = ExtensionsTr.Translate("Path");
            public const string Name = "Path";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }
        
        public static class From
        {
            /// <summary>
            /// The header reads "Read From" while the column Name stays "From", so lookups by Name
            /// must use the short form.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Read From");
            public const string Name = "From";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
        }
        public static class DataType
        {
            public static readonly string Header = ExtensionsTr.Translate("Data Type");
            /// <summary>
            /// DataType is stored as a plain string, not as an enumerated value.
            /// </summary>
            public const string Name = "DataType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }
    }
}
