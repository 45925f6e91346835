/*
 * Defines two column sets. ResponseMapDataSetColumn has seven string columns at Index 0 to 6,
 * covering response parameters, their class property and type, and a mapping status.
 * ResponseMapListDataSetColumn has a single ClassName column at Index 0. As elsewhere, each nested
 * class holds a translated Header, the column Name, the value type and the position, and the
 * Header text can differ from the Name.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ResponseMapDataSetColumn
    {
        public static class ParameterName
        {
            /// <summary>
            /// The Header shows "Response Parameter" while the Name stays "ParameterName", the Name
            /// shared with the other parameter sets.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Response Parameter");
            public const string Name = "ParameterName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }

        public static class ParameterType
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Type");
            public const string Name = "ParameterType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }

        public static class ParameterDescColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Description");
            public const string Name = "Description";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
        }

        public static class ParameterSubType
        {
            public static readonly string Header = ExtensionsTr.Translate("Sub-Type");
            public const string Name = "ParameterSubType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }

        public static class ClassProperty
        {
            public static readonly string Header = ExtensionsTr.Translate("Class Property");
            public const string Name = "ClassProperty";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 4;
        }

        public static class ClassPropertyType
        {
            public static readonly string Header = ExtensionsTr.Translate("Class Property Type");
            /// <summary>
            /// The Name is "ClassPropertyType", unlike ExportMappingDataSetColumn, whose class
            /// property type column is named "PropertyType".
            /// </summary>
            public const string Name = "ClassPropertyType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 5;
        }

        public static class MapStatus
        {
            public static readonly string Header = ExtensionsTr.Translate("Mapping Status");
            /// <summary>
            /// MapStatus is stored as a string, not as a Boolean.
            /// </summary>
            public const string Name = "MapStatus";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 6;
        }
    }
    /// <summary>
    /// A separate single-column set whose ClassName column is shown under the header "Mapped
    /// Class".
    /// </summary>
    public static class ResponseMapListDataSetColumn
    {
        public static class ClassName
        {
            public static readonly string Header = ExtensionsTr.Translate("Mapped Class");
            public const string Name = "ClassName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }
    }
}
