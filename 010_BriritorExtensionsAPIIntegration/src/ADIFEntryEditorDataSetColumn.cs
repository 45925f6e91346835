/*
 * Describes the six columns of the ADIF entry editor data set. Each nested class holds one
 * column's display Header, internal Name, value type and zero-based Index. Index values run from 0
 * to 5 with no gaps, so code that builds or reads rows by position depends on this order, and
 * changing one Index means checking every other column here.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ADIFEntryEditorDataSetColumn
    {
        public static class FieldPath
        {
            /// <summary>
            /// Header is a static readonly field, so Translate runs once, when this nested class is
            /// first initialized, and every later read returns that same string.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("FieldPath");
            public const string Name = "FieldPath";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }
        public static class FieldName
        {
            public static readonly string Header = ExtensionsTr.Translate("Field Name");
            public const string Name = "FieldName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }
        public static class MappingPath
        {
            public static readonly string Header = ExtensionsTr.Translate("Field Mapping Path" +
                "");
            public const string Name = "MappingPath";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
        }
        public static class PropertyName
        {
            public static readonly string Header = ExtensionsTr.Translate("Property Name");
            public const string Name = "PropertyName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }
        public static class Include
        {
            public static readonly string Header = ExtensionsTr.Translate("Include");
            public const string Name = "Include";
            /// <summary>
            /// Include is the only Boolean column in this set; the other five hold strings.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;
            public const int Index = 4;
        }
        public static class DataType
        {
            public static readonly string Header = ExtensionsTr.Translate("Data Type");
            public const string Name = "DataType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 5;
        }
    }
}
